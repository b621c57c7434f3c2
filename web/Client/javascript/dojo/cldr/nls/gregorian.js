define({ root:
({
	"eraAbbr": [ "BCE", "CE" ],
	"dateFormat-full": "y MMMM d, EEEE",
	"dateFormat-long": "y MMMM d",
	"dateFormat-medium": "y MMM d",
	"dateFormat-short": "y-MM-dd",
	"timeFormat-full": "HH:mm:ss zzzz",
	"timeFormat-long": "HH:mm:ss z",
	"timeFormat-medium": "HH:mm:ss",
	"timeFormat-short": "HH:mm",
	"dateTimeFormat-medium": "{1} {0}",
	"field-day": "Day",
	"field-month": "Month",
	"field-year": "Year"
})
,
	"de": true
});
