/*
 * Plays a full-screen intro movie with its audio and hides the cursor. After 61.5 s, or on any key
 * or click, the picture and movie audio fade out while ambient audio starts. Once both reach zero,
 * the movie stops and the object is deactivated.
 */
using UnityEngine;
using System.Collections;

public class IntroScript : MonoBehaviourBase
{
    [SerializeField]
    private MovieTexture movieTexture;

    [SerializeField]
    private AudioSource movieAudio;

    [SerializeField]
    private AudioSource ambientAudio;

    private Color fadeColour = new Color(1f, 1f, 1f, 1f);

    void Awake()
    {
        
    }

    void Start()
    {
        this.movieTexture.Play();
        // Example: music 0.8 and master 1 give 0.4.
        this.movieAudio.volume = 0.5f * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
        this.movieAudio.time = 0;
        this.movieAudio.Play();

        Screen.showCursor = false;

        StartCoroutine(StopMovie());
    }

    private IEnumerator StopMovie()
    {
        // Fades slowly at 0.3 per second, about 3.3 s from full.
        yield return new WaitForSeconds(61.5f);

        Skip(0.3f);
    }

    void OnGUI()
    {
        GUI.color = fadeColour;
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), movieTexture, ScaleMode.ScaleAndCrop);
    }

    void Update()
    {
        if (Input.anyKeyDown || Input.GetMouseButtonDown(0))
        {
            Skip();
        }
    }

    /// <summary>
    /// Stops any running coroutine, including the timed stop and any earlier fade, before starting
    /// a new fade. The default speed of 5 takes about 0.2 s.
    /// </summary>
    private void Skip(float speed = 5f)
    {
        StopAllCoroutines();
        Screen.showCursor = true;
        StartCoroutine(FadeOut(speed));
    }

    private IEnumerator FadeOut(float speed)
    {
        ambientAudio.Play();

        while (true)
        {
            fadeColour.a = Mathf.Max(0, fadeColour.a - speed * Time.deltaTime);
            movieAudio.volume = Mathf.Max(0, movieAudio.volume - speed * Time.deltaTime);

            // Mathf.Max clamps at 0, so exact equality is reached.
            if (fadeColour.a == 0f && movieAudio.volume == 0f)
            {
                break;
            }

            yield return null;
        }

        this.movieTexture.Stop();
        this.movieAudio.Stop();
        this.gameObject.SetActive(false);
        movieAudio.gameObject.SetActive(false);
    }
}
