/*
 * Interface holding a SimulateEngine reference, with string write and read calls.
 */
namespace ArduinoVP
{
    public interface ISimulateHardware
    {
        SimulateEngine GetSimulateEngine();

        void SetSimulateEngine(SimulateEngine simEng);

        void Sim_HW_Write(string data);

        string Sim_HW_Read();
    }
    
}
