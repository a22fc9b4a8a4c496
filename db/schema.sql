-- Base de datos del batch desatendido (PostgreSQL): una tabla por lo que guarda, y las filas de configuracion
-- que leen los pasos (ruta_salida, moneda_administradora).

-- Carpeta de salida de los informes por administradora (0 general, 3 Visa, 8 tuya, 9 Cabal).
CREATE TABLE ruta_salida (
    administradora integer PRIMARY KEY,
    ruta varchar(500) NOT NULL
);

INSERT INTO ruta_salida (administradora, ruta) VALUES
    (0, '/var/tmp/batchdesatendido/general'),
    (3, '/var/tmp/batchdesatendido/visa'),
    (8, '/var/tmp/batchdesatendido/tuya'),
    (9, '/var/tmp/batchdesatendido/cabal');

CREATE TABLE prestamo_tasa_cero (
    nro_prestamo integer PRIMARY KEY,
    nro_cuenta varchar(20) NOT NULL,
    nro_documento varchar(15) NOT NULL,
    apellido_nombre varchar(100) NOT NULL,
    fecha_alta date NOT NULL,
    cantidad_cuotas integer NOT NULL,
    cuotas_pagas integer NOT NULL,
    sucursal integer NOT NULL,
    importe numeric(15,2) NOT NULL,
    fecha_vencimiento date NOT NULL
);

-- Acreditaciones y consumos de la tarjeta alimentaria por localidad.
CREATE TABLE rendicion_nacion_cabal (
    fecha date NOT NULL,
    localidad varchar(100) NOT NULL,
    monto_mes numeric(15,2) NOT NULL,
    monto_acreditado numeric(15,2) NOT NULL,
    monto_consumido numeric(15,2) NOT NULL,
    cantidad integer NOT NULL
);

-- Cabecera mensual de la Planilla 1 (periodo: primer dia del mes).
CREATE TABLE rendicion_total_cabal (
    periodo date PRIMARY KEY,
    fecha1 varchar(20) NOT NULL,
    fecha2 varchar(20) NOT NULL,
    fecha3 varchar(20) NOT NULL,
    monto1 numeric(15,2) NOT NULL,
    monto2 numeric(15,2) NOT NULL,
    monto3 numeric(15,2) NOT NULL,
    monto4 numeric(15,2) NOT NULL,
    monto5 numeric(15,2) NOT NULL,
    monto6 numeric(15,2) NOT NULL,
    monto7 numeric(15,2) NOT NULL,
    monto8 numeric(15,2) NOT NULL,
    monto9 numeric(15,2) NOT NULL,
    monto10 numeric(15,2) NOT NULL,
    monto11 numeric(15,2) NOT NULL,
    cantidad1 integer NOT NULL,
    cantidad2 integer NOT NULL
);

CREATE TABLE transaccion_cabal (
    fecha date NOT NULL,
    nro_tarjeta varchar(19) NOT NULL,
    comercio varchar(100) NOT NULL,
    importe numeric(15,2) NOT NULL
);

CREATE TABLE movimiento_pasivo_visa (
    fecha date NOT NULL,
    cod_conciliacion integer NOT NULL,
    cod_evevi integer NOT NULL,
    importe numeric(15,2) NOT NULL
);

CREATE TABLE feriado (
    fecha date PRIMARY KEY
);

CREATE TABLE tipo_producto_recargable (
    administradora integer NOT NULL,
    cod_orisol integer NOT NULL,
    nom_arch_ext_informe varchar(100) NOT NULL,
    PRIMARY KEY (administradora, cod_orisol)
);

CREATE TABLE tarjeta_recargable (
    fecha date NOT NULL,
    administradora integer NOT NULL,
    cod_orisol integer NOT NULL,
    nro_tarjeta varchar(19) NOT NULL,
    apellido_nombre varchar(100) NOT NULL,
    importe numeric(15,2) NOT NULL
);

CREATE TABLE cuenta_orden (
    fecha date NOT NULL,
    cuenta varchar(20) NOT NULL,
    importe numeric(15,2) NOT NULL
);

CREATE TABLE moneda_administradora (
    moneda_origen varchar(3) NOT NULL,
    moneda_destino varchar(3) NOT NULL
);

INSERT INTO moneda_administradora (moneda_origen, moneda_destino) VALUES ('USD', 'ARS');

CREATE TABLE cotizacion_bcra (
    fecha date NOT NULL,
    moneda_origen varchar(3) NOT NULL,
    moneda_destino varchar(3) NOT NULL,
    cotizacion numeric(15,6) NOT NULL,
    usuario varchar(50) NOT NULL
);

CREATE TABLE cotizacion_taltatix (
    fecha date NOT NULL,
    moneda_origen varchar(3) NOT NULL,
    moneda_destino varchar(3) NOT NULL,
    compra numeric(15,6) NOT NULL,
    venta numeric(15,6) NOT NULL,
    usuario varchar(50) NOT NULL
);

CREATE TABLE cobranza_core (
    fecha date NOT NULL,
    usuario varchar(50) NOT NULL
);

CREATE TABLE archivo_recibido (
    fecha date NOT NULL,
    nombre varchar(200) NOT NULL,
    procesado boolean NOT NULL
);
