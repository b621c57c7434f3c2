define({
	"dateFormat-medium": "dd.MM.y",
	"field-day": "Tag",
	"field-month": "Monat",
	"field-year": "Jahr"
});
