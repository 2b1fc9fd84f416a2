/// <summary>
/// Base of every event sent through CX_EventSystem.
/// </summary>
public abstract class CX_Event
{
    protected CX_Event()
    {
    }
}
