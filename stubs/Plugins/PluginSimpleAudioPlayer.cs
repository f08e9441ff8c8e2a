// Stand-in for the Plugin.SimpleAudioPlayer package (the device's speaker), which NuGet does not
// serve here: it reads the loaded sound and reports on the console what it plays.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
    }

    public class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        byte[] sound;

        public bool Load(Stream audioStream)
        {
            var buffer = new MemoryStream();
            audioStream.CopyTo(buffer);
            sound = buffer.ToArray();
            return true;
        }

        public void Play()
        {
            if (sound != null)
                Console.WriteLine("Sound: played " + sound.Length + " bytes");
        }
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayer();
    }
}
