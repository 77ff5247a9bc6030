// Stand-in: Android.Media.ToneGenerator (the phone's speaker: a played tone is announced, so the device can show it).
namespace Android.Media
{
    using System;

    public enum Stream
    {
        Notification = 5,
    }

    public enum Tone
    {
        PropBeep = 24,
    }

    public class ToneGenerator
    {
        public ToneGenerator(Stream streamType, int volume)
        {
        }

        /// <summary>Stand-in: raised when a tone plays.</summary>
        public static event EventHandler<Tone> TonePlayed;

        public bool StartTone(Tone toneType, int durationMs)
        {
            TonePlayed?.Invoke(this, toneType);
            return true;
        }
    }
}
