namespace Rallatro.UI {
	/// <summary>
	/// Делегат для обработки действия над несколькими объектами.
	/// </summary>
	public delegate void MultipleObjectActionHandler(int actionId, params object[] target);
}
