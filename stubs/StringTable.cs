/*
 * Stand-in for the program's hidden string table. It decodes nothing: Get returns the number itself
 * as text, which matches no real file extension and is no address.
 */
using System.Globalization;

namespace Editor
{
  internal static class StringTable
  {
    public static string Get(int id) => id.ToString(CultureInfo.InvariantCulture);
  }
}
