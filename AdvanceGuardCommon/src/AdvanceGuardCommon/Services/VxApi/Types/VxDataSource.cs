/*
 * Wraps an SDK DataSource and exposes its type, cast to Primitives.DataSourceTypes, along with its
 * number, name and host device id as read-only properties; DeviceId is null when there is no host
 * device.
 */
using VxSdkNet;

namespace AdvanceGuardCommon.Services.VxApi.Types
{
    public class VxDataSource
    {
        private readonly DataSource _dataSource;

        public Primitives.DataSourceTypes Type => (Primitives.DataSourceTypes)_dataSource.Type;

        public int Number => _dataSource.Number;

        public string Name => _dataSource.Name;

        public string DeviceId => _dataSource.HostDevice?.Id;

        public VxDataSource(DataSource dataSource)
        {
            _dataSource = dataSource;
        }
    }
}
