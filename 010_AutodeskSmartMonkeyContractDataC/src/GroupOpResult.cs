/*
 * Outcome of a group operation: a success flag, a message and a captured SystemException, kept in
 * private fields behind plain get and set properties with no checks.
 */
using System;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// Provide operation result about Group like add or remove
    /// </summary>
    public class GroupOpResult
    {
        private bool m_opResult;
        private string m_opMessage;
        /// <summary>
        /// Only exceptions derived from SystemException fit here; the class is not a data contract.
        /// </summary>
        private SystemException m_exception;

        public bool OpResult
        {
            get { return m_opResult; }
            set { m_opResult = value; }
        }

        public string OpMessage
        {
            get { return m_opMessage; }
            set { m_opMessage = value; }
        }

        public SystemException Exception
        {
            get { return m_exception; }
            set { m_exception = value; }
        }
    }
}
