// Stand-in for FullSerializer: the outcome of a serializer call.
using System;

namespace FullSerializer
{
    public struct fsResult
    {
        private readonly string error;

        private fsResult(string error)
        {
            this.error = error;
        }

        internal static readonly fsResult Success = new fsResult(null);

        internal static fsResult Fail(string error)
        {
            return new fsResult(error);
        }

        /// <summary>
        /// Throws when the call failed (this stand-in gives no warnings).
        /// </summary>
        public fsResult AssertSuccessWithoutWarnings()
        {
            if (error != null)
            {
                throw new Exception(error);
            }
            return this;
        }
    }
}
