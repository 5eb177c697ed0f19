/*
 * Returns a fresh random Guid on each call through IGuidCreator.
 */
using System;

namespace Utility
{
    public class GuidCreator : IGuidCreator
    {
        public Guid NewGuid()
        {
            return Guid.NewGuid();
        }
    }
}
