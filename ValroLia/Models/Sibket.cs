/*
 * Sibket record as read from the sibkets endpoint, with its posting date, media file references,
 * featured flag and nested teacher.
 */
using System;

namespace ValroLia.Models
{
    public class Sibket
    {
        public int id { get; set; }
        public string title { get; set; }
        public DateTime dateposted { get; set; }
        public string audiofile { get; set; }
        public string videofile { get; set; }
        public string banner { get; set; }
        public bool featured { get; set; }
        public Teacher teacher { get; set; }
    }
}
