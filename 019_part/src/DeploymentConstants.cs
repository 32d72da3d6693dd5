/*
 * Supplies shared static strings resolved from embedded string lookups, including a product path
 * and a log file path derived from it.
 */
using System.Linq;
using System.Text;
using System.Windows.Forms;

using PrivaLio.GPO;
using PrivaLio;

public static class DeploymentConstants
{
  public static string productName = EmbeddedStrings.GetString(-1869980888);
  public static string configBasePath = EmbeddedStrings.GetString(-1869980914);
  public static string[] searchPaths = new string[]
          {
          EmbeddedStrings.GetString(-1869980828)
          };
  /// <summary>
  /// Field initializers run in declaration order, so productName is already set when this
  /// concatenation runs, and productPath is set before logFilePath uses it.
  /// </summary>
  public static string productPath = string.Concat(EmbeddedStrings.GetString(-1869980803), productName);
  public static string logFilePath = string.Concat(productPath, EmbeddedStrings.GetString(-1869980834));
}
