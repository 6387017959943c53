/*
 * Keeps contacts in the generic repository with no behaviour of its own.
 */
namespace Autodesk.SmartMonkey.DB
{
    using Autodesk.SmartMonkey.Contract.DataContracts;
    using Autodesk.SmartMonkey.DBAPI;

    [System.Serializable()]
    public class ContactCache : RepositoryBase<ContactDecorator, ContactDTO>
    {
    }
}
