namespace Sfo.Api
{
    /// <summary>
    /// Reference counted resource.
    /// </summary>
    public abstract class RefDisposable<T> : RefDisposable where T : RefDisposable<T>
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        protected RefDisposable()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Return reference to current instance. Use for safer cast code path.
        /// </summary>
        /// <returns>Current instance.</returns>
        public T ObtainRef()
        {
            // Counts the new reference before handing it out, so the caller must Release it. For a
            // class declared as Derived : RefDisposable<Derived>, the cast returns this instance.
            this.Obtain();
            return this as T;
        }
        #endregion
    }
}
