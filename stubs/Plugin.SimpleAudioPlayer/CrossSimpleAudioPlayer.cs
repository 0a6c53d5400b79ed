// Stand-in for Plugin.SimpleAudioPlayer: a player with no sound device; a host may take what it plays.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool IsPlaying { get; }

        bool Load(Stream audioStream);

        void Play();

        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        // The host's sound output gets the loaded bytes on each Play; without one nothing sounds.
        public static Action<byte[]> Output { get; set; }

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayer();
    }

    class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        byte[] sound;

        public bool IsPlaying { get; private set; }

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
                return false;
            using (var memory = new MemoryStream())
            {
                audioStream.CopyTo(memory);
                sound = memory.ToArray();
            }
            return sound.Length > 0;
        }

        // plays to the end at once: there is no device to wait for
        public void Play()
        {
            if (sound == null)
                return;
            IsPlaying = true;
            CrossSimpleAudioPlayer.Output?.Invoke(sound);
            IsPlaying = false;
        }

        public void Stop() => IsPlaying = false;
    }
}
