namespace BradaTra
{
    /// <summary>
    /// Event Entity
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Event Id.
        /// </summary>
        public int Id;
        /// <summary>
        /// Event Content, e.g. 'Launch',...
        /// </summary>
        public string Content;
        /// <summary>
        /// sTime,timestamp.
        /// </summary>
        public long StartAt;
        /// <summary>
        /// After this event started,how long it last for.
        /// </summary>
        public long Duration;
    }
    /// <summary>
    /// Numbered event kinds; the values start at 1, so 0 matches no member. Track methods take a
    /// plain int id, so this enum is never enforced here.
    /// </summary>
    public enum XwEventType
    {
        Launch = 1,
        Login = 2,
        EnterPage = 3,
        StayPage = 4,
        ClickButton = 5,
        Awake = 6,
        UseSkill = 7,
        UseApp = 8,
        EnterBackground = 9,
        ExitBackground = 10,
    }
}
