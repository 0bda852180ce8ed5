# CPUE standardization by GLM. The program replaces %WS% with the workbook's folder and evaluates
# this script one line at a time, so each line is a complete R expression.
dat <- read.delim("%WS%GOT LOT.txt", header = TRUE)
dat$Year <- factor(dat$Year); dat$Month <- factor(dat$Month); dat$Area <- factor(dat$Area)

# GLM of log(CPUE + 10% of the mean CPUE) on year, month and area
cst <- 0.1 * mean(dat$CPUE)
model <- glm(log(CPUE + cst) ~ Year + Month + Area, family = gaussian, data = dat)
write.csv(anova(model, test = "F"), "%WS%ANOVA and r2 GOT LOT.csv")
cat("\"r2\",", 1 - model$deviance / model$null.deviance, "\n", sep = "", file = "%WS%ANOVA and r2 GOT LOT.csv", append = TRUE)

# Standardized CPUE by year, at the most frequent month and area, with 95% confidence limits
mostFrequent <- function(x) names(which.max(table(x)))
pred <- predict(model, newdata = data.frame(Year = levels(dat$Year), Month = mostFrequent(dat$Month), Area = mostFrequent(dat$Area)), se.fit = TRUE)
year <- as.integer(levels(dat$Year)); obs <- as.vector(tapply(dat$CPUE, dat$Year, mean))
std <- exp(pred$fit) - cst; lower <- exp(pred$fit - qnorm(0.975) * pred$se.fit) - cst; upper <- exp(pred$fit + qnorm(0.975) * pred$se.fit) - cst
est <- data.frame(Year = year, "Observed CPUE" = obs, "Standardized CPUE" = std, "Lower 95%CI" = lower, "Upper 95%CI" = upper, check.names = FALSE)
write.csv(est, "%WS%Standardized CPUE0.1mean(CPUE) GOT LOT.csv", row.names = FALSE, na = "")

# Plots
win.metafile("%WS%plot.emf", width = 7, height = 5, pointsize = 12)
plot(year, obs, type = "b", pch = 1, ylim = range(0, obs, lower, upper, na.rm = TRUE), xlab = "Year", ylab = "CPUE", main = "Observed and standardized CPUE")
lines(year, std, type = "b", pch = 16, col = "red"); suppressWarnings(arrows(year, lower, year, upper, angle = 90, code = 3, length = 0.05, col = "red"))
legend("topright", c("Observed CPUE", "Standardized CPUE (95% CI)"), pch = c(1, 16), lty = 1, col = c("black", "red"), bty = "n")
dev.off()
win.metafile("%WS%hist.emf", width = 7, height = 5, pointsize = 12)
hist(residuals(model), main = "Histogram of residuals", xlab = "Residuals")
dev.off()
win.metafile("%WS%qqplot.emf", width = 7, height = 5, pointsize = 12)
qqnorm(residuals(model)); qqline(residuals(model))
dev.off()
