/*
 * Describes one selectable language: its LCID, description, culture name and selected flag.
 */
namespace ConsentModule.Models
{
    public class Language
    {      
        public int LCID { get; set; }

        public string Description { get; set; }

        public string Culture { get; set; }

        public bool IsSelected { get; set; }   
    }
}
