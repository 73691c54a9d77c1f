using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ArduinoVP.Utils
{
    public class ImpObservableCollection<T> : ObservableCollection<T>
    {
        public T[] ToArray()
        {
            T[] array = new T[Count];
            CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Removes each item; the collection may be one that the removals change.
        /// </summary>
        public void RemoveRange(ICollection<T> items)
        {
            foreach (T item in new List<T>(items))
            {
                Remove(item);
            }
        }
    }
}
