/*
 * Gives access to the client's embedded images through a ResourceManager, created on first use,
 * that is bound to the "Rallatro.UI.Properties.Resources" resource set of this assembly.
 */
using System.Drawing;
using System.Resources;

namespace Rallatro.UI.Properties
{
	/// <summary>
	/// Ресурсы клиента (изображения из Resources.resx).
	/// </summary>
	internal static class Resources
	{
		private static ResourceManager resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				// The manager is created on first access and reused by every later lookup.
				if (resourceManager == null)
					resourceManager = new ResourceManager("Rallatro.UI.Properties.Resources", typeof(Resources).Assembly);
				return resourceManager;
			}
		}

		/// <summary>
		/// Значок поиска.
		/// </summary>
		internal static Bitmap find
		{
			// The cast assumes the "find" entry holds a Bitmap.
			get { return (Bitmap)ResourceManager.GetObject("find"); }
		}
	}
}
