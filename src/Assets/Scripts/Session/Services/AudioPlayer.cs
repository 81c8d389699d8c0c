/*
 * Plays a ball-ready sound only while the UI toggle is on. Volume and toggle state are restored
 * from PlayerPrefs on Awake and saved on OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Velsalio.Services
{
    public class AudioPlayer : MonoBehaviour
    {
        [SerializeField] private Toggle ballReadySoundToggle;
        [SerializeField] private Slider ballReadySoundSlider;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip readyClip;
        private void Awake()
        {
            // Defaults are half volume and sound on; the slider is set from the restored volume
            // rather than read back from it.
            audioSource.volume = PlayerPrefs.GetFloat("Volume", 0.5f);
            ballReadySoundToggle.isOn = PlayerPrefs.GetInt("IsOn", 1) == 1;
            ballReadySoundSlider.value = audioSource.volume;
            audioSource.clip = readyClip;
        }
        public void PlayReadySound()
        {
            if (ballReadySoundToggle.isOn)
            {
                audioSource.Play();
            }
        }
        public void Stop()
        {
            audioSource.Stop();
        }
        /// <summary>
        /// Changes only the live source; the value is saved to PlayerPrefs when the component is
        /// disabled.
        /// </summary>
        public void SetVolume(float volume)
        {
            audioSource.volume = volume;
        }
        public void OnDisable()
        {
            PlayerPrefs.SetFloat("Volume", audioSource.volume);
            PlayerPrefs.SetInt("IsOn", ballReadySoundToggle.isOn ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
