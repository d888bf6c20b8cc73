-- Sample rows for ./run: 15 of this year up to today, for two people, and one of last year.
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 15)
INSERT INTO HumOverTime
SELECT 'Y', printf('OT%03d', i), 1, CASE i % 3 WHEN 0 THEN 'E002' ELSE 'E001' END,
    strftime('%Y%m%d', max(date('now', 'localtime', '-' || (i * 6) || ' days'), date('now', 'localtime', 'start of year'))),
    '18:00', '20:30', 2.5, 0
FROM n;
INSERT INTO HumOverTime VALUES ('Y', 'OT000', 1, 'E001', strftime('%Y%m%d', 'now', 'localtime', 'start of year', '-1 day'), '18:00', '20:00', 2, 0);
