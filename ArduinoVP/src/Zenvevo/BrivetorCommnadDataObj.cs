namespace ArduinoVP.Zenvevo
{
    /// <summary>
    /// One command to the build server, sent as the JSON body of an HTTP POST.
    /// </summary>
    public class BrivetorCommnadDataObj
    {
        public const string JOB_LOGIN = "login";
        public const string JOB_BEAT = "beat";
        public const string JOB_BUILD = "build";
        public const string JOB_LOGOUT = "logout";

        public string Cmd { get; set; }
        public string SerialCode { get; set; }
        public string MacAddr { get; set; }
        public string LocalAddr { get; set; }
        public string SessionID { get; set; }

        /// <summary>
        /// The generated source of a build.
        /// </summary>
        public string Source { get; set; }
    }
}
