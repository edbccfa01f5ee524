/// <summary>
/// These are all the possible variable replacements used by chat messages:
/// OTHER_PRIMARY_SINGLE
/// The name of the agent specified as primary or, if none, the first available subject for an agent type subject.
/// </summary>
public enum ChatVariables
{
	/// <summary>
	/// Placeholders substituted into chat text. SINGLE and MULTIPLE pick the singular or plural
	/// form, and PRIMARY and SECONDARY pick which subject is used.
	/// </summary>
	OTHER_PRIMARY_SINGLE,
	OTHER_PRIMARY_MULTIPLE,
	OTHER_SECONDARY_SINGLE,
	OTHER_SECONDARY_MULTIPLE,
	/// <summary>
	/// Pronoun variants follow the agent's pronoun group, for example he, she or they.
	/// </summary>
	OTHER_PRIMARY_HE_SHE_THEY,
	OTHER_PRIMARY_HIS_HER_THEIR,
	OTHER_PRIMARY_HEIS_SHEIS_THEYARE,
	OTHER_SECONDARY_HE_SHE_THEY,
	OTHER_SECONDARY_HIS_HER_THEIR,
	OTHER_SECONDARY_HEIS_SHEIS_THEYARE,
	ITEM_PRIMARY_SINGLE,
	ITEM_PRIMARY_MULTIPLE,
	ITEM_SECONDARY_SINGLE,
	ITEM_SECONDARY_MULTIPLE,
	PARTITION_PRIMARY_SINGLE,
	PARTITION_PRIMARY_MULTIPLE,
	PARTITION_SECONDARY_SINGLE,
	PARTITION_SECONDARY_MULTIPLE,
	OTHER_PRIMARY_NAME_AND_RANK

}
