/*
 * Property bag for CourseID, S_Age, S_Product and SerialCode; the detect window reads its product,
 * serial code and course.
 */
namespace ArduinoVP
{
    public class AuthorizData
    {
        public int CourseID { get; set; }
        public string S_Age { get; set; }
        public string S_Product { get; set; }
        public string SerialCode { get; set; }
    }
}
