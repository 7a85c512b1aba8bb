/*
 * Exposes an async result's response code and an attached state object.
 */
using System;

public interface IAsyncResult
{
    int ResponseCode { get; }
    object AsyncState { get; }
}
