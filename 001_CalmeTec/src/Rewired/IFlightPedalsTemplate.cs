using UnityEngine;
using UnityEngine.Serialization;

namespace Rewired {
    #region Interface

    /// <summary>
    /// Template for a pedal controller: two pedal axes plus a slide axis, all read-only.
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {
        /// <summary>
        /// The left pedal axis.
        /// </summary>
        IControllerTemplateAxis leftPedal {
            get;
        }

        /// <summary>
        /// The right pedal axis.
        /// </summary>
        IControllerTemplateAxis rightPedal {
            get;
        }

        /// <summary>
        /// The slide axis.
        /// </summary>
        IControllerTemplateAxis slide {
            get;
        }
    }
    #endregion
}
