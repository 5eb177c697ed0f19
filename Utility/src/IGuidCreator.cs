/*
 * Declares Guid creation so new identifiers come through one interface.
 */
using System;

namespace Utility
{
    public interface IGuidCreator
    {
        Guid NewGuid();
    }
}
