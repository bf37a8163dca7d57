using AutoRip ;
using System;

namespace IxroVex.Favorites
{
    /// <summary>
    /// Represents a base view model for a favorite list.
    /// </summary>
    public class FavoriteList : FavoriteListInterface, IEquatable<FavoriteListInterface>
    {
        #region Variables

        private string name;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance of the FavoriteList class.
        /// </summary>
        public FavoriteList(string name)
        {
            this.name = name;

            FavoritesCount = 0;
            IsSelectable = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the favorite list.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets or sets the favorites count.
        /// </summary>
        public int FavoritesCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the object is selectable.
        /// </summary>
        public bool IsSelectable { get; set; }

        #endregion

        #region Equals

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">Object to compare with current object.</param>
        /// <returns>True, if compared objects are the same.</returns>
        public virtual bool Equals(FavoriteListInterface obj)
        {
            // A null argument throws instead of returning false.
            if (obj == null)
                throw new NullReferenceException();

            // Lists match by name alone, ignoring case, so two lists whose names differ only in
            // case are treated as equal.
            if (String.Compare(Name, obj.Name, true) == 0)
                return true;

            return false;
        }

        #endregion
    }
}
