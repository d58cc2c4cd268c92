namespace Messages
{
	/// <summary> Sent by the Clock to the Referee when the time of a half is up. </summary>
	public class TimeUp : ProcMessage { }
}
