namespace Game
{
	public class Tactic
	{
		public TacticID ID;
		public string name;
	}
}
