/*
 * Marks a plain text talk message and adds nothing to its base.
 */
using System;

namespace Autodesk.SmartMonkey.DBAPI
{
    [System.Serializable]
    public class TextMessageDecorator : TalkMessageDecoratorBase
    {
    }
}
