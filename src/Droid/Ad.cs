/*
 * Data holder for one advertisement: optional title and description, an image address and a target
 * address.
 */
namespace DRAROLIO.Jack.Mobile.Droid
{
    public class Ad
    {
        public string Title { get; set; }

        public string Description
        {
            get; 
            set; 
        }

        public string PhotoUrl
        {
            get; 
            set; 
        }

        public string Url
        {
            get; 
            set; 
        }

    }
}
