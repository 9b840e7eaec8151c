/*
 * Carries one typed payload, stored with SetData and read back with GetData.
 */
namespace PrireNia.Common.Services.Ipc.Interfaces
{
    public interface IIpcDataPack
    {
        T GetData<T>();

        void SetData<T>(T data);
    }
}
