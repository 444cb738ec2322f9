/*
 * Models the user-information reply as a data contract and exposes it through IUserInformation.
 * Profile, plan, billing and card data map directly to JSON names. Port entries are deserialized
 * as concrete PortInfo items into a ParentChildList and read back as IPortInfo through that same
 * list object. Init must run before the serializer assigns portInformation, so both the
 * constructor and the OnDeserializing hook call it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Pritenex.Internal
{
    [DataContract]
    internal class GetUserInfoResponse : BaseResponse, IUserInformation
    {
        /// <summary>
        /// Holds the port entries: PortInformation reads its Parent side, and the serializer reads
        /// and writes its Child side.
        /// </summary>
        private ParentChildList<IPortInfo, PortInfo> _portInfo;


        public GetUserInfoResponse()
        { Init(); }
        

        [DataMember(Name="profile")]
        public Profile Profile { get; set; }

        [DataMember(Name="planInformation")]
        public PlanInformation PlanInformation { get; set; }

        [DataMember(Name="billingInformation")]
        public BillingInformation BillingInformation { get; set; }

        [IgnoreDataMember]
        public IList<IPortInfo> PortInformation { get { return _portInfo.Parent; } }

        [DataMember(Name = "cardInfo")]
        public CreditCard CardInfo { get; set; }


        /// <summary>
        /// Kept private so callers see only the interface-typed list; DataContractSerializer still
        /// reads and writes private members marked DataMember.
        /// </summary>
        [DataMember(Name="portInformation")]
        private IList<PortInfo> PortInformationSerializable
        {
            get { return _portInfo.Child; }
            set { _portInfo.Child = value; }
        }


        /// <summary>
        /// These explicit implementations return the concrete objects typed as their interfaces, so
        /// a field missing from the JSON comes back as null.
        /// </summary>
        IProfile IUserInformation.Profile { get { return Profile; } }
        IPlanInformation IUserInformation.PlanInformation { get { return PlanInformation; } }
        IBillingInformation IUserInformation.BillingInformation { get { return BillingInformation; } }
        ICreditCard IUserInformation.CardInfo { get { return CardInfo; } }


        private void Init()
        {
            _portInfo = new ParentChildList<IPortInfo, PortInfo>();
        }

        /// <summary>
        /// The serializer skips constructors, so without this hook _portInfo would be null when the
        /// portInformation setter runs.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        { Init(); }
    }
}
