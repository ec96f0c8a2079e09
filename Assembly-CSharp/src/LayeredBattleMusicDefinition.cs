/*
 * Battle music definition whose two attributes give the Timeline layer values used when battle
 * music starts in deployment or in battle.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Audio;

[XmlRoot("LayeredBattleMusic")]
[XmlType("LayeredBattleMusic")]
public class LayeredBattleMusicDefinition : LayeredMusicDefinition
{

    [XmlAttribute("TimelineDeploymentStartThresold")]
    public float TimelineDeploymentStartThresold { get; private set; }

    [XmlAttribute("TimelineBattleStartThresold")]
    public float TimelineBattleStartThresold { get; private set; }
}
