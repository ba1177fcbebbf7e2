/*
 * Hands out one shared instance of each repository service through a lazily created singleton. The
 * map is filled once at construction and nothing changes it afterwards, so every GetService call
 * for the same interface returns the same object.
 */
using System;
using System.Collections.Generic;
using HighWayIot.Repository.service.Impl;

namespace HighWayIot.Repository.service
{
    /// <summary>
    /// 服务注册：每个接口一个实现
    /// </summary>
    public sealed class RegisterServices
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance only once, even when several
        /// threads ask at the same moment.
        /// </summary>
        private static readonly Lazy<RegisterServices> lazy = new Lazy<RegisterServices>(() => new RegisterServices());

        public static RegisterServices Instance
        {
            get { return lazy.Value; }
        }

        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>
        {
            { typeof(IBaseBomInfoService), new BaseBomInfoServiceImpl() },
            { typeof(ICodeBindingRecordServices), new CodeBindingRecordServicesImpl() },
            { typeof(IBaseMaterialInfoService), new BaseMaterialInfoServiceImpl() },
            { typeof(IBaseSpaceInfoService), new BaseSpaceInfoServiceImpl() },
            { typeof(IBaseSpaceDetailService), new BaseSpaceDetailServiceImpl() },
            { typeof(IRealTaskInfoService), new RealTaskInfoServiceImpl() },
            { typeof(ISysUserInfoService), new SysUserInfoServiceImpl() },
            { typeof(IProductPlanInfoService), new ProductPlanInfoServiceImpl() },
            { typeof(IExecutePlanInfoService), new ExecutePlanInfoServiceImpl() }
        };

        private RegisterServices() { }

        public T GetService<T>()
        {
            // Asking for an interface that is not in the map throws KeyNotFoundException rather
            // than returning null.
            return (T)services[typeof(T)];
        }
    }
}
