/*
 * Event data carrying one newly received talk message.
 */
using System;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey
{
	public class ReceiveNewMsgArgs : EventArgs
	{
		public TalkMessageDecoratorBase msg;
	}
}
