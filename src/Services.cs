/*
 * Holds the log and serialization services given at construction, plus a map from service type to
 * instance that AddService fills.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 由Launch启动时统一创建所有Service
/// 目前包括Log/Resource/Serialize/Setting等系列
/// 全局统一访问
/// </summary>
public class Services
{
    public ILogService mLogService;
    public ISerializeService mSerializeService;
    private readonly Dictionary<Type, object> mServiceMap = new Dictionary<Type, object>();
    
    public Services(ILogService logService, ISerializeService serializeService)
    {
        this.mLogService = logService;
        this.mSerializeService = serializeService;
    }

    public void AddService<T>(T service)
    {
        // The key is the compile-time type T. Adding a second service under the same T throws
        // ArgumentException.
        mServiceMap.Add(typeof(T), service);
    }
}
