namespace PelvaNix.Bloxels.DataStructures
{
	/// <summary>
	/// Lays story text out in lines as a bubble shows it: a line break starts a new line, and a
	/// line longer than StoryText.MAX_CHARACTERS_PER_LINE wraps after its last space (or,
	/// with no space, before the character that does not fit).
	/// </summary>
	public static class StoryTextValidator
	{
		/// <summary>
		/// Fills the buffer with the character and line of each character of the text, up to the
		/// buffer's length.
		/// </summary>
		public static void PopulateCharacterInfo(string text, CharacterInfo[] buffer)
		{
			int line = 0, lineStart = 0, lastSpace = -1;
			int length = System.Math.Min(text.Length, buffer.Length);

			for (int i = 0; i < length; i++)
			{
				char c = text[i];
				buffer[i].character = c;
				buffer[i].lineNumber = line;

				if (c == '\n')
				{
					line++;
					lineStart = i + 1;
					lastSpace = -1;
					continue;
				}

				if (c == ' ')
				{
					lastSpace = i;
				}

				if (i - lineStart + 1 > StoryText.MAX_CHARACTERS_PER_LINE)
				{
					line++;
					if (lastSpace > lineStart)
					{
						for (int j = lastSpace + 1; j <= i; j++)
						{
							buffer[j].lineNumber = line;
						}
						lineStart = lastSpace + 1;
					}
					else
					{
						buffer[i].lineNumber = line;
						lineStart = i;
					}
					lastSpace = -1;
				}
			}
		}
	}
}
