/*
 * Names the result formats, JSON or String, that are passed to RestManager calls.
 */
using System;

namespace RentaRo.Api.Managers
{
    public enum ResultType
    {
        JSON,
        String,
    }
}
