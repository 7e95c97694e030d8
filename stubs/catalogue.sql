-- The pack catalogue (lib 67) that SMBarcode's stand-in reads; ids agree with stubs/knowledge.json (pack id = 670000000 + id).
CREATE DATABASE IF NOT EXISTS umkb CHARACTER SET utf8mb4;
USE umkb;
DROP TABLE IF EXISTS lib_67;
CREATE TABLE lib_67 (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL,
  gtin VARCHAR(32) NULL,
  manufacturer VARCHAR(128) NULL,
  country VARCHAR(64) NULL,
  dosage_id INT UNSIGNED NULL,
  dosage_value DOUBLE NULL,
  pack_qty INT UNSIGNED NULL
) CHARACTER SET utf8mb4;
INSERT INTO lib_67 (id, name, gtin, manufacturer, country, dosage_id, dosage_value, pack_qty) VALUES
  (1, 'Парацетамол таблетки 500 мг №10', '4607001000011', 'Фармстандарт', 'Россия', 1, 500, 10),
  (2, 'Парацетамол таблетки 200 мг №20', '4607001000028', 'Озон', 'Россия', 2, 200, 20),
  (3, 'Ибупрофен таблетки 400 мг №20', '8600001000035', 'Hemofarm', 'Сербия', 3, 400, 20),
  (4, 'Ибупрофен таблетки 200 мг №50', '4607001000042', 'Озон', 'Россия', 2, 200, 50),
  (5, 'Аспирин таблетки 500 мг №20', '4008500000059', 'Bayer', 'Германия', 1, 500, 20);
CREATE USER IF NOT EXISTS 'aupload'@'localhost' IDENTIFIED BY 'aupload';
CREATE USER IF NOT EXISTS 'aupload'@'127.0.0.1' IDENTIFIED BY 'aupload';
GRANT ALL ON umkb.* TO 'aupload'@'localhost';
GRANT ALL ON umkb.* TO 'aupload'@'127.0.0.1';
