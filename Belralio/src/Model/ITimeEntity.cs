using System;

namespace Belralio.Model {
    /// <summary>
    /// A model containing a DateTime entry.
    /// </summary>
    public interface ITimeEntity {

        /// <summary>
        /// Gets the time entry.
        /// </summary>
        /// <value>The time.</value>
        DateTime Time {
            // Only a getter, so implementers decide whether and how the time can change.
            get;
        }

    }
}
