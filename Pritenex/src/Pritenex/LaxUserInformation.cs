using Pritenex.Internal;
using System;
using System.Collections.Generic;

namespace Pritenex
{
    #region Profile

    /// <summary>
    /// User profile details held by the service.
    /// </summary>
    public interface IProfile
    {
        string TelephoneNumber { get; }

        string FirstName { get; }

        string LastName { get; }

        string Email { get; }

        bool EmailVerified { get; }

        string MobilePhone { get; }

        string City { get; }

        string State { get; }

        string Country { get; }

        string Company { get; }
    }
    #endregion

    #region PlanInformation

    /// <summary>
    /// The plan the user is subscribed to.
    /// </summary>
    public interface IPlanInformation
    {
        string Product { get; }
        string PlanType { get; }
        string PlanDescription { get; }
    }

    #endregion

    #region PortInformation

    /// <summary>
    /// State of a number port request; the dates are null until each stage occurs.
    /// </summary>
    public interface IPortInfo
    {
        string TelephoneNumber { get; }
        string Status { get; }
        DateTime? RequestDate { get; }
        DateTime? CommitDate { get; }
    }

    #endregion
    /// <summary>
    /// Everything the service reports about the user, grouped into sections.
    /// </summary>
    public interface IUserInformation
    {
        /// <summary>
        /// Gets the user profile.
        /// </summary>
        /// <value>The user profile.</value>
        IProfile Profile { get; }

        /// <summary>
        /// Gets the plan information.
        /// </summary>
        /// <value>The plan information.</value>
        IPlanInformation PlanInformation { get; }

        /// <summary>
        /// Gets the billing information.
        /// </summary>
        /// <value>The billing information.</value>
        IBillingInformation BillingInformation { get; }

        /// <summary>
        /// Gets the port information.
        /// </summary>
        /// <value>The port information.</value>
        IList<IPortInfo> PortInformation { get; }

        /// <summary>
        /// Gets the card information.
        /// </summary>
        /// <value>The card information.</value>
        ICreditCard CardInfo { get; }
    }
}
