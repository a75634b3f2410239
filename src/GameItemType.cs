/// <summary>
/// The kind of a drop, prop or shop item. GameItemTools.getItemType maps the server's item keys to it.
/// </summary>
public enum GameItemType
{
	None,
	Unknow,
	General,					// general
	GeneralFragment,			// genSp
	Equip,						// equip
	EquipPiece,					// eqSp
	Gem,						// gem
	Gem_Blue,					// gem_blue
	Gem_Zi,						// gem_zi
	Gold,						// gold
	Wood,						// stock
	Food,						// food
	Exp,						// exp
	Fp,							// fp
	SoulGreen,					// wuhunN
	SoulBlue,					// wuhunR
	SoulPurple,					// wuhunS
	GenExpPk,					// genExpPk
	FoodPk,						// foodPk
	GoldPk,						// goldPk
	StockPk,					// stockPk
	BlueGeneralPieceBox,		// genSpRPk
	PurpleGeneralPieceBox,		// genSpSPk
	SecretShopKey,				// rfShop
	Coupon,						// couponPk
	EnlistKey,					// enlistPk
	HongBao,					// redGift
	EquipStoneN,				// eqStoneN
	EquipStoneR,				// eqStoneR
	EquipStoneS,				// eqStoneS
	ClanScore,					// score_cl
	ClanCwar_score,				// cwar_score
	VipDj,						// vip0Pk .. vip10Pk
	ChgName,					// chgName
	LanBoxPk,					// lanBoxPk
	ZiBoxPk,					// ziBoxPk
}
