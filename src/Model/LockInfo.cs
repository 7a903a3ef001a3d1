/*
 * Holds one lock status reading: an error code plus battery, bolt, clock, lock bar and door
 * states.
 */
namespace DraraRen.Model;

public class LockInfo
{
    public int ErrorCode { get; set; }
    public BatteryLevel BatteryLevel { get; set; }
    public BoltError BoltError { get; set; }
    public ClockState ClockState { get; set; }
    public LockBarState LockBarState { get; set; }
    public DoorState DoorState { get; set; }

    public LockInfo()
    {
    }
}
