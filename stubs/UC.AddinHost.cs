// Replaces the client's library UC.AddinHost (which no registry serves). SmartBusyLogic stands in
// for the client's call diversion: the telephony server is not here, so it logs what it would do.
using System.Threading.Tasks;
using UC.Common;
using UC.Common.Extensions;
using UC.Common.Logging;

namespace UC.AddinHost
{
  /// <summary>
  /// What the client offers its add-ins.
  /// </summary>
  public interface IAddinHost
  {
    Presence Availability { get; }

    /// <summary>
    /// Sets the presence and returns the availability that was in force before.
    /// </summary>
    Task<Availability> ChangeAvailability(Availability availability);

    void MakeCall(string number, bool video);

    void AnswerRingingCall();

    void HangupFirstCall();

    void RecordSuspend();

    void RecordResume();
  }

  public class Presence
  {
    public Availability Availability { get; set; }
  }
}

namespace UC.AddinHost.Misc
{
  /// <summary>
  /// Diverts calls to Destination while the user is in a meeting.
  /// </summary>
  public class SmartBusyLogic
  {
    public SmartBusyLogic(IAddinHost addinHost)
    {
    }

    public bool WhenOnMeeting { get; set; }

    public string Destination { get; set; }

    public bool IsEnabled
    {
      get { return this.WhenOnMeeting; }
    }

    public bool IsValid
    {
      get { return !this.Destination.IsNullOrEmpty(); }
    }

    /// <summary>
    /// True while calls are diverted.
    /// </summary>
    public bool WasBusy { get; private set; }

    public Task Update(Availability availability)
    {
      if (availability != Availability.InMeeting || !this.IsEnabled || !this.IsValid)
        return this.Disable();
      Logger.Debug("Calls diverted to " + this.Destination);
      this.WasBusy = true;
      return Task.CompletedTask;
    }

    public Task Disable()
    {
      Logger.Debug("Calls no longer diverted");
      this.WasBusy = false;
      return Task.CompletedTask;
    }
  }
}
