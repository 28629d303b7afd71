// Stand-in for Google.Apis.Calendar.v3 (the Calendar API client library), which no registry here
// serves. Built on the served Google.Apis BaseClientService and ClientServiceRequest, so the two
// list requests make the real REST calls through the service's authorised HttpClient. Only what
// the Google Calendar plug-in calls is here.
using Google.Apis.Services;

namespace Google.Apis.Calendar.v3;

public class CalendarService : BaseClientService
{
    public CalendarService(Initializer initializer) : base(initializer)
    {
        CalendarList = new CalendarListResource(this);
        Events = new EventsResource(this);
        BaseUri = GetEffectiveUri(BaseUriOverride, "https://www.googleapis.com/calendar/v3/");
    }

    public class Scope
    {
        public const string CalendarEventsReadonly = "https://www.googleapis.com/auth/calendar.events.readonly";
        public const string CalendarCalendarlistReadonly = "https://www.googleapis.com/auth/calendar.calendarlist.readonly";
    }

    public override string Name => "calendar";
    public override string BaseUri { get; }
    public override string BasePath => "calendar/v3/";
    public override IList<string> Features => Array.Empty<string>();

    public virtual CalendarListResource CalendarList { get; }
    public virtual EventsResource Events { get; }
}
