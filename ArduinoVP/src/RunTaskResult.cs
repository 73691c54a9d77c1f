/*
 * Outcome of a task's most recent RunTaskProcess call, kept in LastRunTaskResult.
 */
namespace ArduinoVP
{
    public enum RunTaskResult
    {
        RTR_Delay,
        RTR_Running,
        RTR_End,
        RTR_Break
    }

    
}
