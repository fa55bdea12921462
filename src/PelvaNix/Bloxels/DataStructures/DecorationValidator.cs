/*
 * Validation rejects a Decoration by throwing ValidationException with a message naming the first
 * rule it breaks. Validate checks all rules together and returns silently on success. Only on
 * failure does it call GetValidationExceptionMessage, which re-checks the same rules in order to
 * pick the message.
 */
namespace PelvaNix.Bloxels.DataStructures
{
    public class ValidationException : System.Exception
    {
        public ValidationException(string message) : base(message)
        {

        }
    }

    /// <summary>
    /// Utility for validating decoration Frame data.
    /// </summary>
    public class DecorationValidator
    {
        public void Validate(Decoration decoration)
        {
            int frameCount = 0;

            if (decoration.Frames != null)
            {
                frameCount = decoration.Frames.Length;
                // Passing requires non-null, non-empty frames, FPS above 0, and an InternalId of
                // at least Decoration.MIN_FPS, which is 1.
                if(frameCount != 0 &&
                   (decoration.FPS != 0 || frameCount <= 1) &&
                    decoration.FPS > 0 &&
                    decoration.InternalId >= Decoration.MIN_FPS)
                {
                    return;
                }
            }

            throw new ValidationException(GetValidationExceptionMessage(decoration));
        }

        private string GetValidationExceptionMessage(Decoration decoration)
        {
            if (decoration.Frames == null)
            {
                return "Frames array is null";
            }

            int frameCount = decoration.Frames.Length;

            if (frameCount == 0)
            {
                return "Frames array is empty";
            }
            
            // Checked before the plain FPS rule, so 3 frames at FPS 0 report "You have no
            // framerate and 3 frame(s)", while 1 frame at FPS 0 falls through to the FPS message.
            if (decoration.FPS == 0 && frameCount > 1)
            {
                return string.Format("You have no framerate and {0} frame(s)", frameCount);
            }

            if (decoration.FPS <= 0)
            {
                return "Frames per second must be greater than 0";
            }

            if (decoration.InternalId < Decoration.MIN_FPS)
            {
                return "Yo' ID is pooop: " + decoration.InternalId;
            }

            // Reaching here means every rule passed, so this must only be called after Validate
            // has found a failure.
            throw new ValidationException("Tried to get validation exception on a valid Decoration");
        }
    }
}
