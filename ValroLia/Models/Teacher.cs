/*
 * Teacher record from the teachers endpoint, plus UserSibket, which wraps a single Sibket for each
 * entry in a user's list.
 */
namespace ValroLia.Models
{
    public class Teacher
    {
        public int id { get; set; }
        public string fullname { get; set; }
        public string ytlink { get; set; }
        public string image { get; set; }
        public int sibketscount {get;set;}
    }

    public class UserSibket
    {
        public Sibket sibket { get; set; }
    }
}
