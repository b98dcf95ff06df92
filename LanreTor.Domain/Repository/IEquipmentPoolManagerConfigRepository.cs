/*
 * Declares config storage with a parameterless GetConfig beside the id-based Get.
 */
using LanreTor.Domain.Model;

namespace LanreTor.Domain.Repository
{
    public interface IEquipmentPoolManagerConfigRepository : IRepository<EquipmentPoolManagerConfig>
    {
        EquipmentPoolManagerConfig GetConfig();
    }
}
