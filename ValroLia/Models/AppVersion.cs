/*
 * Version record returned by GetAppVersion, with current and minimum version strings.
 */
namespace ValroLia.Models
{
 public class AppVersion
 {
  public int id { get; set; }
  public string name { get; set; }
  public string currentversion { get; set; }
  public string mimimumversion { get; set; }
 }
}
