using System;
using SQLite;

namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// News item as returned by the news API and cached by DatabaseManager, newest Date first.
    /// </summary>
    public class News : IEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public DateTime Date { get; set; }
    }
}
