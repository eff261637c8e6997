/*
 * Defines a base view whose Init runs Awake then Start; every hook is an empty virtual for
 * subclasses to override.
 */
using UnityEngine;

namespace Avatar
{
    public class BaseView
    {

        public virtual void Init()
        {
            Awake();
            Start();
        }

        public virtual void Awake()
        {

        }

        public virtual void Start()
        {

        }

        public virtual void Update()
        {

        }

        public virtual void Dispose()
        {

        }
    }

}
