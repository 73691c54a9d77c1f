using System.IO;

namespace ArduinoVP
{
    /// <summary>
    /// A project put aside: its file name, and the scratch file its content is saved to until it
    /// is taken back.
    /// </summary>
    public class ProjectNameObj
    {
        public string Filename { get; private set; }
        public string TempFilename { get; private set; }

        public void SetProjectName(string name)
        {
            Filename = name;
            TempFilename = Path.Combine(CommonDataObj.BUILD_DIR, "stash_" + System.Guid.NewGuid().ToString("N") + ".fco");
        }
    }
}
