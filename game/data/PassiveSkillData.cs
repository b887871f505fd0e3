/*
 * Passive skill record that only forwards its dictionary to SkillCommonData's constructor.
 */
namespace game.data
{
    public class PassiveSkillData : SkillCommonData
    {
        public PassiveSkillData(System.Collections.Generic.Dictionary<string, object> data) : base(data)
        {
        }
    }
}
