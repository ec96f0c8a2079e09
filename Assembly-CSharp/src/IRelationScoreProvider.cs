/*
 * Exposes a sequence of DiplomaticRelationScore.ModifiersData entries through MofifiersDatas.
 */
using System.Collections.Generic;

public interface IRelationScoreProvider
{
    IEnumerable<DiplomaticRelationScore.ModifiersData> MofifiersDatas { get; }
}
