namespace ArduinoVP.Zenvevo
{
    /// <summary>
    /// The build server's answer to a command.
    /// </summary>
    public class ResponseDataObj
    {
        public const int CODE_OK = 0;

        public int Code { get; set; }
        public string Cmd { get; set; }

        /// <summary>
        /// The session granted by a login, as "key-hash".
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// The firmware of a build: the Base64 of the gzipped Intel hex file.
        /// </summary>
        public string HexFile { get; set; }
    }
}
