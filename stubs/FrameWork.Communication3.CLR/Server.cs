// Stand-in for the product's messaging between processes on one machine (outside code that can't
// be had). A server named N takes the messages that other processes leave as *.xml files in the
// spool folder <temp>/communication3/N (characters not allowed in a file name become '_'), and
// hands each to its handler's ProcessXml on a background thread. A sender writes the file under
// another extension and renames it to .xml once complete.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace FrameWork.Communication3.CLR
{
    /// <summary>A message received by a Server.</summary>
    public class Xml
    {
        private readonly string m_Data;

        public Xml(string data)
        {
            m_Data = data;
        }

        public string GetDataString()
        {
            return m_Data;
        }
    }

    /// <summary>The handler of the messages that a Server receives.</summary>
    public abstract class CommunicationsServerInterface
    {
        public abstract void ProcessXml(Xml message);
    }

    public class Server
    {
        private const int POLL_MILLISECONDS = 100;
        private readonly CommunicationsServerInterface m_Handler;

        public string SpoolFolder { get; private set; }

        public Server(string name, CommunicationsServerInterface handler)
        {
            m_Handler = handler;
            string folderName = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            SpoolFolder = Path.Combine(Path.GetTempPath(), "communication3", folderName);
            Directory.CreateDirectory(SpoolFolder);
            new Thread(Run) { IsBackground = true, Name = "Communication3:" + name }.Start();
        }

        private void Run()
        {
            while (true)
            {
                string[] files;
                try
                {
                    files = Directory.GetFiles(SpoolFolder, "*.xml").OrderBy(f => File.GetCreationTimeUtc(f)).ToArray();
                }
                catch (Exception)
                {
                    files = new string[0];
                }
                foreach (string file in files)
                {
                    try
                    {
                        string data = File.ReadAllText(file);
                        File.Delete(file);
                        m_Handler.ProcessXml(new Xml(data));
                    }
                    catch (Exception)
                    {
                        // A malformed message, or one its handler rejects, is dropped.
                        try { File.Delete(file); } catch (Exception) { }
                    }
                }
                Thread.Sleep(POLL_MILLISECONDS);
            }
        }
    }
}
