namespace MisaFen
{
    /// <summary>
    /// Singleton for plain classes (no GameObject): the instance is created on first use of
    /// Instance and lives until the process ends.
    /// </summary>
    public class DetachedSingleton<T> where T : class, new()
    {
        private static T the_instance = null;

        public static T Instance
        {
            get
            {
                if (the_instance == null)
                {
                    the_instance = new T();
                }
                return the_instance;
            }
        }
    }
}
