/*
 * Wraps the greetings of a greetings reply. The JSON greetings array becomes GreetingEntry objects
 * through a private property, and callers read them as IGreeting through Greetings.
 */
namespace Pritenex.Internal
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    internal class GetGreetingsResponse : BaseResponse, IGreetings
    {
        private ParentChildList<IGreeting, GreetingEntry> _greetings;

        public GetGreetingsResponse()
        {
            Init();
        }

        [IgnoreDataMember]
        public IList<IGreeting> Greetings
        {
            get { return _greetings.Parent; }
        }

        [DataMember(Name = "greetings")]
        private IList<GreetingEntry> GreetingsJson
        {
            get { return _greetings.Child; }
            set { _greetings.Child = value; }
        }

        private void Init()
        {
            _greetings = new ParentChildList<IGreeting, GreetingEntry>();
        }

        /// <summary>
        /// The constructor is bypassed during deserialization, so Init runs here to keep _greetings
        /// non-null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Init();
        }
    }
}
