// 天气：random 由布局或房间随机决定，specific 使用房间指定的灯光
public enum Daytime
{
    daylight,
    night,
    rainy,
    random,
    specific,
}
