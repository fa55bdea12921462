/*
 * Holds a level's rain and snow particle systems, registering itself as GameState's current
 * weather in Initialize and clearing that on disable. Initialize stops both systems and sizes and
 * places their emitters for the level width and view. StartRain, StartSnow and StopWeather then
 * switch between them, and each start stops the other system.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public class WeatherFX : MonoBehaviour
    {
        [SerializeField] ParticleSystem _rainParticles;
        [SerializeField] ParticleSystemRenderer _rainRenderer;
        [SerializeField] ParticleSystem _snowParticles;
        [SerializeField] ParticleSystemRenderer _snowRenderer;

        bool _isTopDown;

        /// <summary>
        /// Emitter widths scale with xSpan: for xSpan 2 the rain line is 52 wide, and snow is a 20
        /// by 20 area top-down or a 52-wide line otherwise.
        /// </summary>
        public void Initialize(int xSpan, bool topDown)
        {
            GameState.Instance.CurrentWeather = this;
            _isTopDown = topDown;



            _rainParticles.Stop();
            _snowParticles.Stop();

            var rainShape = _rainParticles.shape;
			rainShape.scale = new Vector3(xSpan * 26, 0, 0);

			var snowShape = _snowParticles.shape;

            if (_isTopDown)
            {
                snowShape.scale = new Vector3(xSpan * 10, xSpan * 10, 0);
			}
            else
            {
				snowShape.scale = new Vector3(xSpan * 26, 0, 0);
			}


            // Top-down places both emitters at Z -7; the side view places them at +7.
            float zAmt = _isTopDown ? -7f : 7f;
            _rainParticles.transform.localPosition = new Vector3(0, 0, zAmt);
            _snowParticles.transform.localPosition = new Vector3(0, 0, zAmt);
        }

        public void OnDisable()
        {
            GameState.Instance.CurrentWeather = null;
        }

        public void StartRain()
        {
            // Stop only halts emission, so snow already falling finishes while rain begins.
            _snowParticles.Stop();
            _rainParticles.Play();

            _rainRenderer.enabled = true;
        }

        public void StartSnow()
        {
            _rainParticles.Stop();
            _snowParticles.Play();

            _snowRenderer.enabled = true;
        }

        public void StopWeather()
        {
            _rainParticles.Stop();
            _snowParticles.Stop();
        }

    }
}
