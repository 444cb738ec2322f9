using System.Threading;

namespace Sfo.Api
{
    /// <summary>
    /// Reference counted resource.
    /// </summary>
    public abstract class RefDisposable : DisposeOnce
    {
        #region Fields

        private int _ref;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        protected RefDisposable()
        {
            // The creator holds the first reference and must Release it like any obtained one.
            _ref = 1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get instance reference count.
        /// </summary>
        public int ReferenceCount
        {
            get { return _ref; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add one to reference count.
        /// </summary>
        /// <returns>Value for instance reference count.</returns>
        public int Obtain()
        {
            return Interlocked.Increment(ref _ref);
        }

        /// <summary>
        /// Release reference and close instance when count reaches zero.
        /// </summary>
        /// <returns>Value for instance reference count.</returns>
        public int Release()
        {
            int count = Interlocked.Decrement(ref _ref);
            // Close runs when the count reaches zero. Extra Release calls drive the count below
            // zero, but Close frees nothing a second time.
            if (count <= 0)
                this.Close();
            return count;
        }

        #endregion
    }
}
