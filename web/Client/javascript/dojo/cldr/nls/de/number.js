define({
	"decimal": ",",
	"group": ".",
	"percentFormat": "#,##0 %",
	"currencyFormat": "#,##0.00 ¤"
});
