/*
 * Exposes a single Invoke(Action) method so that the dispatcher can be substituted.
 */
using System;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// WPFのDispatcher操作をカプセル化するインターフェイス
    /// </summary>
    public interface IDispatcherWrapper
    {
        void Invoke(Action action);
    }
}
