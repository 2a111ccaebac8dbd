namespace Rallatro.UI {
	/// <summary>
	/// Типы объектов в системе RALLATRO
	/// </summary>
	public enum ObjectType {
		/// <summary>
		/// Узел
		/// </summary>
		Node,
		/// <summary>
		/// Энергообъект
		/// </summary>
		MeasurePoint
	}

}
