namespace TalreTix
{
	/// <summary> サービスの停止要因がここに入る </summary>
	public enum StopTrigger { None, System, User, Update, Remove };
}
