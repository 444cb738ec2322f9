/*
 * Named contact provider with sync and refresh calls; GetLatest returns IContactOutput records and
 * CreateContact takes an IContactInput.
 */
using System.Collections.Generic;

namespace Pritenex
{
    public interface IContactsSource
    {
        string Name { get; }

        void BeginSync();
        void EndSync();
        void Refresh();

        ICollection<IContactOutput> GetLatest();

        void CreateContact(IContactInput input);
    }
}
