/*
 * Defines a plain serializable exception that carries only an optional message.
 */
using System;

namespace QuaveBex.utils;

[Serializable]
public class Error : Exception
{
    public Error()
    {
    }

    

    public Error(string message) : base(message)
    {
    }
}
