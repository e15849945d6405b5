using UnityEngine;

/// <summary>
/// Effects on sourceMain, reel stops on sourceStop and music on sourceBG. The option's switch
/// (GlobalManager.sound_trigger) keeps new effects from starting and mutes every source.
/// </summary>
public class Sound : MonoBehaviour {
    public AudioSource sourceMain;
    public AudioSource sourceStop;
    public AudioSource sourceBG;
    public AudioClip[] audioClips;

    private bool soundOn = true;

    void Start () {
        ApplyTrigger ();
    }

    void Update () {
        // Applied only when the switch changes, so a mute set by Stage (back to lobby) is kept.
        if (soundOn != GlobalManager.sound_trigger) {
            ApplyTrigger ();
        }
    }

    void ApplyTrigger () {
        soundOn = GlobalManager.sound_trigger;
        if (sourceMain != null) sourceMain.mute = !soundOn;
        if (sourceStop != null) sourceStop.mute = !soundOn;
        if (sourceBG != null) sourceBG.mute = !soundOn;
    }

    public void PlaySound (int i) {
        Play (sourceMain, i);
    }

    public void PlayStopSound (int i) {
        Play (sourceStop, i);
    }

    void Play (AudioSource source, int i) {
        if (!GlobalManager.sound_trigger || source == null) {
            return;
        }
        if (audioClips == null || i < 0 || i >= audioClips.Length) {
            return;
        }
        source.clip = audioClips [i];
        source.Play ();
    }
}
