/*
 * Plain data shapes for an advert and for a user record pairing an advert id with a last-seen
 * time.
 */
using System;
namespace ValroLia.Models
{
  public class Advert 
  {
    public int id { get; set; }
    public string title { get; set; }
    public string banner { get; set; }
    public string link { get; set; }
    public string description { get; set; }
  }

  public class UserAdvert
  {
    public int adid { get; set; }
    public DateTime lastseen { get; set; }
  }
}
