/*
 * Maps a configuration type to a new menu builder: "xml", "json" and "db" each get their own
 * builder, matched case-sensitively; null, empty or any other text returns null.
 */
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.QBView.Factory
{
	public sealed class MenuBuilderFactory
	{
		private MenuBuilderFactory() { }

		public static IMenuBuilder GetMenuBuilder(string configType)
		{
			if (string.IsNullOrEmpty(configType))
				return null;

			if (configType.Equals("xml"))
				return new XmlMenuBuilder();

			if (configType.Equals("json"))
				return new JsonMenuBuilder();

			if (configType.Equals("db"))
				return new DbMenuBuilder();

			return null;
		}
	}
}
