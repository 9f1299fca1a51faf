    /// <summary>
    /// An internal class whose only member is an empty public constructor.
    /// </summary>
    internal class resfinder
    {
        public resfinder()
        {
        }
    }
