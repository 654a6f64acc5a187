/*
 * Adds a YahooSkin object, created with each instance, to the partial AbstractGetYahoo class.
 */
namespace カブラウザもどき
{
	public abstract partial class AbstractGetYahoo : Web 
	{
		protected YahooSkin ys = new YahooSkin();
	}
}
