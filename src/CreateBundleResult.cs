/*
 * Outcome of building an AssetBundle from memory: response code, caller state, id and the bundle.
 */
using System;
using UnityEngine;

class CreateBundleResult : IAsyncResult
{
    public int ResponseCode { set; get; }

    public object AsyncState { set; get; }

    public string Id { set; get; }

    public AssetBundle Bundle { set; get; }
}
