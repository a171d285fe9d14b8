/*
 * Carries a loaded result of type T with an optional error, left null when the constructor gets
 * none.
 */
using System;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class DataLoadedEventArgs<T> : EventArgs
    {
        public DataLoadedEventArgs(T result, Exception error = null)
        {
            this.Result = result;
            this.Error = error;
        }
        public T Result { get; set; }
        public Exception Error { get; set; }
    }
}
