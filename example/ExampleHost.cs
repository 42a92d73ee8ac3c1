// Stands in for the client that loads the add-ins: it writes every call and presence change to the
// console. Presence starts Available.
using System;
using System.Threading.Tasks;
using UC.AddinHost;
using UC.Common;

namespace UC.Addins.Windows.Example
{
  public class ExampleHost : IAddinHost
  {
    /// <summary>
    /// The property is get-only, but the Presence it returns is mutable: ChangeAvailability and the
    /// tests write its Availability in place, so anyone holding this object sees each change.
    /// </summary>
    public Presence Availability { get; } = new Presence() { Availability = UC.Common.Availability.Available };

    public Task<Availability> ChangeAvailability(Availability availability)
    {
      // The current value is read before the write so the returned task carries the availability
      // in force before the call; from the start, ChangeAvailability(Inactive) returns Available
      // in an already completed task.
      Availability previous = this.Availability.Availability;
      this.Availability.Availability = availability;
      Console.WriteLine("Presence: " + availability);
      return Task.FromResult(previous);
    }

    public void MakeCall(string number, bool video)
    {
      Console.WriteLine("Make call: " + number + (video ? " (video)" : ""));
    }

    public void AnswerRingingCall()
    {
      Console.WriteLine("Answer the ringing call");
    }

    public void HangupFirstCall()
    {
      Console.WriteLine("Hang up the first call");
    }

    public void RecordSuspend()
    {
      Console.WriteLine("Suspend recording");
    }

    public void RecordResume()
    {
      Console.WriteLine("Resume recording");
    }
  }
}
