using System.Globalization;

namespace RestSharp.Contrib
{
    internal class Helpers
    {
        /// <summary>Gets an <see cref="CultureInfo.InvariantCulture"/> <see cref="CultureInfo"/> instance.</summary>
		public static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;
    }
}
