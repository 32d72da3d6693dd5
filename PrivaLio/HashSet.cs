namespace PrivaLio
{
    /// <summary>
    /// Set of values that can copy itself; 002's event groups and 020's audit settings use it.
    /// </summary>
    public class HashSet<T> : System.Collections.Generic.HashSet<T>
    {
        public object Clone()
        {
            HashSet<T> copy = new HashSet<T>();
            copy.UnionWith(this);
            return copy;
        }
    }
}
