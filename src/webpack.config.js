const path = require('path');

module.exports = {
    mode: 'development',
    entry: './ClientApp/boot.js',
    output: {
        path: path.join(__dirname, 'wwwroot', 'dist'),
        filename: 'main.js',
        publicPath: '/dist/'
    }
};
