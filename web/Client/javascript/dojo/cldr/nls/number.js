define({ root:
({
	"decimal": ".",
	"group": ",",
	"list": ";",
	"percentSign": "%",
	"plusSign": "+",
	"minusSign": "-",
	"exponential": "E",
	"perMille": "‰",
	"infinity": "∞",
	"nan": "NaN",
	"decimalFormat": "#,##0.###",
	"scientificFormat": "#E0",
	"percentFormat": "#,##0%",
	"currencyFormat": "¤ #,##0.00"
})
,
	"de": true
});
