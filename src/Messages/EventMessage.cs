namespace Messages
{
	/// <summary> A message that EventsManager delivers to the Referee on the step of its frame. </summary>
	public class EventMessage : ProcMessage
	{
		public int frame;
	}
}
