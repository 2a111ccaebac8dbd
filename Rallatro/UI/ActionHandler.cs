namespace Rallatro.UI {
	/// <summary>
	/// Делегат для обработки действия над отдельным объектом.
	/// </summary>
	public delegate void ActionHandler(int actionId, object target);
}
