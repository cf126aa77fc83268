/*
 * Collects disposable objects handed to Add or AddThis and disposes them together when this
 * component is disposed, so a form or designer container can own their lifetimes through one
 * object. A failure in one disposal is logged as a warning and the remaining items are still
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NLog;

namespace Mivoto.Components
{
    public class AutoDisposer : Component
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private List<IDisposable> list = new List<IDisposable>();

        public AutoDisposer()
        {

        }

        public AutoDisposer(IContainer container)
            : this()
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
        }

        /// <summary>
        /// Returns the same item, so a construction can be wrapped inline, as in `var x =
        /// disposer.Add(new Foo())`. Adding one object twice makes it disposed twice.
        /// </summary>
        public T Add<T>(T item) where T : IDisposable
        {
            list.Add(item);
            return item;
        }

        /// <summary>
        /// Returns this disposer instead of the item, so several registrations can be chained.
        /// </summary>
        public AutoDisposer AddThis(IDisposable item)
        {
            list.Add(item);
            return this;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                foreach (var x in list)
                {
                    try
                    {
                        x.Dispose();
                    }
                    catch (Exception e)
                    {
                        logger.Warn(e, "Dispose failure");
                    }
                }
                // Emptying the list makes a second Dispose call skip these items.
                list.Clear();
            }
        }
    }
}
