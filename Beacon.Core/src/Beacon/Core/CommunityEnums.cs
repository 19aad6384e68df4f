/*
 * Enumerations for community goals and queries: goal state and type, the metric asked about, the
 * range and the result mode. CommunityQueryMetric starts with None, so a defaulted metric is None.
 */
namespace Beacon.Core;

public enum CommunityGoalState { Active, Completed, Ended }
public enum CommunityGoalType { NewcomersCameBack, NewcomersBecameRegular, CurrentRegulars, LongTimeReturns }
public enum CommunityQueryMetric { None, FirstSeen, LastSeen, SessionCount, Appearances, SeenBefore, NewPeople, CameBack, Regulars, LongTimeReturns, ComebackRateByLiveType, WatchTime, Comments, Shares, Gifts, Follows, Subscriptions, TreasureChests, Joins }
public enum CommunityRange { Last7Days, Last30Days, Last90Days, AllTime }
public enum CommunityResultMode { Matching, MostQuery, Top }
