/*
 * Gives each subclass T one shared instance, made through Activator on the first read of Instance.
 * The setter replaces it, and setting null makes the next read create a new one.
 */
using System;

namespace MELDERIX
{
    class ISingleton<T> where T : ISingleton<T>, new()
    {
        static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Activator.CreateInstance<T>();
                }
                return instance;
            }
            set
            {
                instance = value;
            }
        }
    }
}
