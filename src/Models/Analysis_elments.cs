/*
 * Holds a name and an array of strings in two public fields.
 */
namespace AMESRestful.Models
{
    public class Analysis_elments
    {
        public string elment_Name;
        public string[] elment_Array;
    }
}
