/*
 * Pairs a group id with its equipment group model, plus an integer data field that starts at 0.
 */
namespace JYCommon
{
    public class EquipGroupInfo
    {
        public EquipGroupInfo(int id, JYModel.sys_EquipGroupModel model)
        {
            this.id = id;
            this.model = model;
        }
        public int id = 0;
        public JYModel.sys_EquipGroupModel model = new JYModel.sys_EquipGroupModel();

        public int data = 0;
    }

}
